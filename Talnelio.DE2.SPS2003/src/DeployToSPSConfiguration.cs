/*
 * Holds the settings for deploying items to a store: the target store, the deploy options and
 * optional mappings for security entities and permissions. The two-argument constructor leaves
 * both mappings null.
 */
using Talnelio.DE2.BusinessLogic;
using Talnelio.DE2.BusinessLogic.Security;

namespace Talnelio.DE2.SPS2003
{
	public struct DeployToSPSConfiguration
	{
		public SPS2003InfoStore		InfoStore;
		public DeployItemsOptions	DeployOptions;
		public SecurityEntityMapping EntitiesMapping;
		public PermissionMapping	PermissionMapping;
		
		public DeployToSPSConfiguration( SPS2003InfoStore infoStore, DeployItemsOptions options ) : this( infoStore, options, null, null )
		{
			
		}

		public DeployToSPSConfiguration( SPS2003InfoStore infoStore, DeployItemsOptions options, SecurityEntityMapping entitiesMapping, PermissionMapping permissionMapping )
		{
			this.InfoStore			= infoStore;
			this.DeployOptions		= options;
			this.EntitiesMapping	= entitiesMapping;
			this.PermissionMapping	= permissionMapping;
		}
	}
}

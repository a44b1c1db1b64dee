namespace Talnelio.Common.RemoteUtils
{
	/// <summary>
	/// Group names given to the content types and site columns the Deployer creates in the
	/// target, by which it recognises them again.
	/// </summary>
	public static class Constants
	{
		public const string DeployerCreatedContentTypeGroup = "Deployer Content Types";
		public const string DeployerCreatedCTFieldGroup = "Deployer Columns";
	}
}

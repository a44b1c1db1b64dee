/*
 * Permission result with group name, type and user name.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 class R_RemoteContentPermission
	{
		public string groupName { get; set; }

		public string type { get; set; }

		public string userNameget { get; set; }

		/// <summary>
		/// Just forwards to userNameget, so both names always hold the same value.
		/// </summary>
		public string userName { get { return userNameget; } set { userNameget = value; } }
	}
}

/*
 * Space result with key, name, type, links, history, description and home page.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteSpace
	{
		public string key { get; set; }

		public string name { get; set; }

		public string type { get; set; }

		public Url _links { get; set; }

		public Historymeta history { get; set; }
		public SpaceDescription description { get; set; }

		/// <summary>
		/// Uses SpaceHomePage, whose id property is named Id, not SpaceHome.
		/// </summary>
		public SpaceHomePage homepage { get; set; }
	}
}

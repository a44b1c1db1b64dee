/*
 * Space model holding id, key, name, type, status, links and permissions, as read by
 * ConfluenceSpaceApi.GetSpace.
 */
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceSpace
	{
		public long id { get; set; }

		public string key { get; set; }

		public string name { get; set; }

		public string type { get; set; }

		/// <summary>
		/// Filled only when the request expands permissions, as GetSpaceWithPermission does.
		/// </summary>
		public ConfluencePermission[] permissions { get; set; }

		public string status { get; set; }
		public Url _links { get; set; }
	}
}

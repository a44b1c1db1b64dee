/*
 * User group result with type, name and links.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteUserGroup
	{
		public string type { get; set; }

		public string name { get; set; }

		public Url _links { get; set; }
	}
}

/*
 * Blog entry summary result with id, title, links and history metadata.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteBlogEntrySummary
	{
		public long id { get; set; }

		public string title { get; set; }

		public Url _links { get; set; }

		public Historymeta history { get; set; }
	}
}

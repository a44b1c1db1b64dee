/*
 * Space summary result with key, name, type and links.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteSpaceSummary
	{
		public string Key { get; set; }

		public string Name { get; set; }

		public string Type { get; set; }

		/// <summary>
		/// Maps the JSON "_links" member onto Links.
		/// </summary>
		[JsonProperty("_links")]
		public Url Links { get; set; }
	}
}

/*
 * Space listing response with space summaries and pagination links.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class SpaceResult
	{
		/// <summary>
		/// Maps the JSON "results" array onto Spaces.
		/// </summary>
		[JsonProperty("results")]
		public R_RemoteSpaceSummary[] Spaces { get; set; }

		[JsonProperty("_links")]
		public Url Links { get; set; }
	}
}

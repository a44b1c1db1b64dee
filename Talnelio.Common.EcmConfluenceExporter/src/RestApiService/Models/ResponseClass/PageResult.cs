/*
 * Response wrapper holding an array of page summary results.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class PageResult
	{
		public R_RemotePageSummary[] results { get; set; }
	}
}

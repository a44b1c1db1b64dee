/*
 * Response wrapper holding an array of group results.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class GroupResut
	{
		public R_Group[] results { get; set; }
	}
}

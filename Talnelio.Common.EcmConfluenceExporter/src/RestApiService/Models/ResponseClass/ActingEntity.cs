/*
 * Response part holding the user results and group results.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	internal class ActingEntity
	{
		public UserResult user { get; set; }

		public GroupResut group { get; set; }
	}

}

/*
 * Response wrapper holding an array of version entries.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class R_Versions
	{
		public R_Version[] results { get; set; }
	}
}

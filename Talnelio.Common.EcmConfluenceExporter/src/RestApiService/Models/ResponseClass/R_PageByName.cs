/*
 * Response wrapper holding an array of full page results.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class R_PageByName 
	{
		public R_RemotePage[] results { get; set; }
	}
}

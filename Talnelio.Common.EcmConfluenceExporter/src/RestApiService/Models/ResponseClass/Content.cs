/*
 * Holds one body representation as a single string value.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class Content
	{
		public string value { get; set; }
	}
}

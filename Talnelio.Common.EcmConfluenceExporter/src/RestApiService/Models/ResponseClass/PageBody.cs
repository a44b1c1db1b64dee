/*
 * Page body that carries its text under the storage representation.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class PageBody
	{
		public Content storage { get; set; }
	}
}

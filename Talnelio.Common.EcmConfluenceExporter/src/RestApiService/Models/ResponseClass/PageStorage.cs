/*
 * Holds a storage representation as a single string value.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class PageStorage
	{
		public string value { get; set; }
	}
}

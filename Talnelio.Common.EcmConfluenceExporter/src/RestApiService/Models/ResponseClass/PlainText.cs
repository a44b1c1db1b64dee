/*
 * Holds a plain-text representation as a single string value.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class PlainText
	{
		public string value { get; set; }
	}
}

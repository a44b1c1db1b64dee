/*
 * Version entry extended with that version's content and links.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class PageHistoryDetails:R_Version
	{
		public PageHistoryContent content { get; set; }
		public Url _links { get; set; }
	}
}

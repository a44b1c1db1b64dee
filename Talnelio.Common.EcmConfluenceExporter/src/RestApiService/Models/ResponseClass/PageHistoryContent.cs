/*
 * Content of one history version: title, status, body, history metadata and space.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class PageHistoryContent
	{
		public string title { get; set; }
		public string status { get; set; }
		public PageBody body { get; set; }
		public Historymeta history { get; set; }
		public PageSpaceWithHistory space { get; set; }
	}
}

/*
 * Space reference with its key, home page and history metadata.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public  class PageSpaceWithHistory
	{
		public string key { get; set; }

		public SpaceHome homepage { get; set; }

		public Historymeta history { get; set; }
	}
}

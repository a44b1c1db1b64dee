/*
 * Space home page reference holding only its numeric id.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class SpaceHome
	{
		public long id { get; set; }
	}
}

/*
 * Home page reference holding only its numeric id.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class SpaceHomePage
	{
		public long Id { get; set; }
	}
}

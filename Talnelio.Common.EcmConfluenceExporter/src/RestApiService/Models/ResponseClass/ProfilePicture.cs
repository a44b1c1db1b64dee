/*
 * Profile picture details: path, width, height and a default-picture flag.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class ProfilePicture
	{
		public string path { get; set; }

		public int width { get; set; }

		public int height { get; set; }

		public bool isDefault { get; set; }
	}
}

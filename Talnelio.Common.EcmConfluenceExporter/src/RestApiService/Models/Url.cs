/*
 * Link set for a resource: self, download, next and web UI.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class Url
	{
		public string self { get; set; }

		public string Download { get; set; }

		public string Next { get; set; }

		public string webui { get; set; }
	}
}

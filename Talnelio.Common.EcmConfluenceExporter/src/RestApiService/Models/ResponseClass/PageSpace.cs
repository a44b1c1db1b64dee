/*
 * Space reference on a page: its key and home page id.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class PageSpace
	{
		public string key { get; set; }

		public SpaceHome homepage { get; set; }
	}
}

/*
 * Full page result adding status, body, space and history to the summary.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemotePage : R_RemotePageSummary
	{
		public string status { get; set; }

		public PageBody body { get; set; }

		public PageSpaceWithHistory space { get; set; }

		public Historymeta history { get; set; }
	}
}

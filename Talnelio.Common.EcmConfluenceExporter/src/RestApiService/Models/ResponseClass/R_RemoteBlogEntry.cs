/*
 * Full blog entry result adding version, body and space to the summary.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteBlogEntry: R_RemoteBlogEntrySummary
	{
		public R_Version version { get; set; }

		public PageBody body { get; set; }

		public PageSpace space { get; set; }
	}
}

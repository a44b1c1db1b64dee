/*
 * Comment result with id, title, links, body, version, history and ancestors.
 */
using Newtonsoft.Json;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteComment
	{
		public long id { get; set; }

		public string title { get; set; }

		public Url _links { get; set; }

		/// <summary>
		/// The body text is read from CommentBody.view, not from a storage representation.
		/// </summary>
		public CommentBody body { get; set; }

		public R_Version version { get; set; }

		public Historymeta history { get; set; }
		/// <summary>
		/// Null unless the response includes ancestors.
		/// </summary>
		public Parents[] ancestors { get; set; }
	}
}

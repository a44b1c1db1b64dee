/*
 * Attachment result with id, type, title, links, extensions, history, version and space.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class R_RemoteAttachment
	{
		public string Id { get; set; }

		public string type { get; set; }

		public string title { get; set; }

		public Url _links { get; set; }

		public AttachmentEtensions extensions { get; set; }

		public Historymeta history { get; set; }

		/// <summary>
		/// R_Version itself holds an R_RemoteAttachment, so an attachment and its version can nest
		/// inside each other.
		/// </summary>
		public R_Version version { get; set; }
		public PageSpaceWithHistory space { get; set; }
	}
}

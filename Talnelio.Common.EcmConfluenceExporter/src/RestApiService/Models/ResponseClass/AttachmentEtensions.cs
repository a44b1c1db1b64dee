/*
 * Extra attachment fields: comment, size in bytes and media type.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class AttachmentEtensions
	{
		public string comment { get; set; }
		public long fileSize { get; set; }
		public string mediaType { get; set; }
	}
}

/*
 * Response wrapper holding an array of attachment results.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class AttachmentResult
	{
		public R_RemoteAttachment[] results { get; set; }
	}
}

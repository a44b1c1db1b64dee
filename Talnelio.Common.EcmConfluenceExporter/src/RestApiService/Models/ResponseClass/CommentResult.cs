/*
 * Response wrapper holding an array of comment results.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class CommentResult
	{
		public R_RemoteComment[] results { get; set; }
	}
}

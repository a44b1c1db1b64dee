/*
 * Response wrapper holding an array of page history versions.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class RemotePageHistoryResult
	{
		public R_Version[] results { get; set; }
	}
}

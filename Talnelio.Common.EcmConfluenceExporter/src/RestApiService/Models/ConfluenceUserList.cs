/*
 * Holds a list of users together with its reported size.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceUserList
	{
		public ConfluenceUserModel[] results { get; set; }

		public long size { get; set; }
	}
}

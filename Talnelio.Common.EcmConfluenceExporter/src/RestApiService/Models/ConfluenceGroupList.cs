/*
 * Holds a list of groups together with its reported size.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceGroupList
	{
		public ConfluenceGroup[] results { get; set; }
		public long size { get; set; }
	}
}

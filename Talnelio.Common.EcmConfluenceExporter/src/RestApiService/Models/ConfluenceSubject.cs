/*
 * Groups the users and groups that a permission applies to.
 */
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceSubject
	{
		public ConfluenceUserList user { get; set; }

		public ConfluenceGroupList group { get; set; }
	}
}

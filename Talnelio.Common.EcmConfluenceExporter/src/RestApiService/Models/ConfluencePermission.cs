/*
 * Describes one permission: its subjects, its operation, and the anonymous and unlicensed access
 * flags.
 */
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluencePermission
	{
		public ConfluenceSubject subjects {get; set;}

		public ConfluenceOperation operation {get; set;}

		public bool anonymousAccess { get; set; }

		public bool unlicensedAccess { get; set; }
	}
}

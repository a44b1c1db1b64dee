/*
 * Pairs an operation name with the target type it applies to.
 */
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceOperation
	{
		public string operation {get; set;}

		public string targetType {get; set;}
	}
}

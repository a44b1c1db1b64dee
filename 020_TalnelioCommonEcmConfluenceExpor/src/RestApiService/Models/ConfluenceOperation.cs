using Talnelio.Common.EcmConfluenceExporter.RestApiService.ItemProprtyClass;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	/// <summary>
	/// The operation allowed and the kind of target it applies to.
	/// </summary>
	public class ConfluenceOperation
	{
		public string operation {get; set;}

		public string targetType {get; set;}
	}
}

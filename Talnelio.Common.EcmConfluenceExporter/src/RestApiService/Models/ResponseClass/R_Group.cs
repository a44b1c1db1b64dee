/*
 * Group result with type and name, stored as public fields.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_Group
	{
		public string type;

		public string name;
	}
}

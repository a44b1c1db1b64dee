/*
 * Space description that carries its text under the plain representation.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class SpaceDescription
	{
		public PlainText plain { get; set; }
	}
}

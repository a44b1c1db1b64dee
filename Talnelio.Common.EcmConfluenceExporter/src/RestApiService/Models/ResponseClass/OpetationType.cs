/*
 * Pairs an operation name with the restrictions attached to it.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	internal class OpetationType
	{
		public string operation { get; set; }

		public ActingEntity restrictions { get; set; }
	}
}

/*
 * Permission result split into read and update operations.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 class RemoteContentPermissionResult
	{
		public OpetationType read { get; set; }

		public OpetationType update { get; set; }
	}
}

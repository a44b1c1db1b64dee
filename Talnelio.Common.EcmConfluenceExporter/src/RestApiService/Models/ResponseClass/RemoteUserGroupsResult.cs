/*
 * Response wrapper holding an array of user groups.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class RemoteUserGroupsResult
	{
		public R_RemoteUserGroup[] results { get; set; }
	}
}

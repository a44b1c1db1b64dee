/*
 * Response wrapper holding an array of user results for a group.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class GroupUserResult 
	{
		public R_RemoteUser[] results { get; set; }
	}
}

/*
 * Response wrapper holding an array of user references.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 internal class UserResult
	{
		public R_User[] results { get; set; }
	}
}

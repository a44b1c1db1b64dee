/*
 * User reference holding only an account id.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class R_User
	{
		public string accountId { get; set; }
	}
}

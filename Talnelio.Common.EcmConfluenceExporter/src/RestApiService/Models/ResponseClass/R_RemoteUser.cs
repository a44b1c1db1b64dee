/*
 * User result with account id, public name, email, account type, profile picture and links.
 */
using Newtonsoft.Json;

namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	 public class R_RemoteUser
	{
		public string accountId { get; set; }

		public string publicName { get; set; }

		public string email { get; set; }

		public string accountType { get; set; }

		public ProfilePicture profilePicture { get; set; }

		public Url _links { get; set; }
	}
}

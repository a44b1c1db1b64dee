/*
 * User model with identity fields and a type string.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models
{
	public class ConfluenceUserModel
	{
		public string type { get; set; }

		public string username { get; set; }

		public string userKey { get; set; }
		public string accountId { get; set; }
		public string email { get; set; }

		public string displayName { get; set; }

		/// <summary>
		/// Exact, case-sensitive match on "known"; a null type returns false.
		/// </summary>
		public bool IsKnownUser()
		{
			return this.type == "known";
		}
	}
}

/*
 * Groups a number of RemoteContentPermission entries under one type string.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteContentPermissionSet
	{
		/// <summary>
		/// Null until assigned; callers that loop over it must check for null first.
		/// </summary>
		private RemoteContentPermission[] contentPermissionsField;

		private string typeField;

		/// <remarks/>
		public RemoteContentPermission[] contentPermissions
		{
			get
			{
				return this.contentPermissionsField;
			}
			set
			{
				this.contentPermissionsField = value;
			}
		}

		/// <remarks/>
		public string type
		{
			get
			{
				return this.typeField;
			}
			set
			{
				this.typeField = value;
			}
		}
	}
}

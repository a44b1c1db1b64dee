/*
 * Data holder for one permission entry: a type string plus a group name and a user name.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteContentPermission
	{
		private string groupNameField;

		/// <summary>
		/// Free-form string; no value is checked or limited.
		/// </summary>
		private string typeField;

		/// <summary>
		/// Both this and groupName may be set or left null; the class does not enforce either.
		/// </summary>
		private string userNameField;

		/// <remarks/>
		public string groupName
		{
			get
			{
				return this.groupNameField;
			}
			set
			{
				this.groupNameField = value;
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

		/// <remarks/>
		public string userName
		{
			get
			{
				return this.userNameField;
			}
			set
			{
				this.userNameField = value;
			}
		}
	}
}

/*
 * Plain data holder for one user's details: email, full name, key, name, profile URL and a profile
 * picture URL. Each property only forwards to its field, and any value not set stays null.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteConfluenceUser
	{
		private string emailField;

		private string fullnameField;

		/// <summary>
		/// Stored as a string with no format check.
		/// </summary>
		private string keyField;

		private string nameField;

		private string urlField;
		/// <summary>
		/// Exposed through the profilepictureurl property, which is declared next to email rather
		/// than with the other properties.
		/// </summary>
		private string profilepictureurlField;

		/// <remarks/>
		public string email
		{
			get
			{
				return this.emailField;
			}
			set
			{
				this.emailField = value;
			}
		}
		public string profilepictureurl
		{
			get
			{
				return this.profilepictureurlField;
			}
			set
			{
				this.profilepictureurlField = value;
			}
		}
		/// <remarks/>
		public string fullname
		{
			get
			{
				return this.fullnameField;
			}
			set
			{
				this.fullnameField = value;
			}
		}
		
		/// <remarks/>
		public string key
		{
			get
			{
				return this.keyField;
			}
			set
			{
				this.keyField = value;
			}
		}

		/// <remarks/>
		public string name
		{
			get
			{
				return this.nameField;
			}
			set
			{
				this.nameField = value;
			}
		}

		/// <remarks/>
		public string url
		{
			get
			{
				return this.urlField;
			}
			set
			{
				this.urlField = value;
			}
		}
	}
}

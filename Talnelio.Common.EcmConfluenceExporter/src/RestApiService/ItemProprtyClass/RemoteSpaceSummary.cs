/*
 * Base space data holder with key, name, type and URL strings; RemoteSpace extends it with the
 * description and home page fields.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public  class RemoteSpaceSummary
	{
		/// <summary>
		/// Stored as given, with no format check.
		/// </summary>
		private string keyField;

		private string nameField;

		/// <summary>
		/// Free-form string; no set of allowed values is enforced here.
		/// </summary>
		private string typeField;

		private string urlField;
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

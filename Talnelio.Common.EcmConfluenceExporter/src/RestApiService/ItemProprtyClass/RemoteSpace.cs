/*
 * Full space data holder that adds a description, the home page id and a space group name to the
 * key, name, type and URL of RemoteSpaceSummary.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public  class RemoteSpace: RemoteSpaceSummary
	{
		private string descriptionField;

		/// <summary>
		/// Holds the home page as a numeric id, not a page object; reads 0 when not set.
		/// </summary>
		private long homePageField;

		private string spaceGroupField;

		/// <remarks/>
		public string description
		{
			get
			{
				return this.descriptionField;
			}
			set
			{
				this.descriptionField = value;
			}
		}

		/// <remarks/>
		public long homePage
		{
			get
			{
				return this.homePageField;
			}
			set
			{
				this.homePageField = value;
			}
		}

		/// <remarks/>
		public string spaceGroup
		{
			get
			{
				return this.spaceGroupField;
			}
			set
			{
				this.spaceGroupField = value;
			}
		}
	}
}

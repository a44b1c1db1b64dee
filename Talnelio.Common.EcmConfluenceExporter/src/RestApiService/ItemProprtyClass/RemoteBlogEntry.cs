/*
 * Blog entry data holder that adds body text and an integer version number to the summary fields
 * inherited from RemoteBlogEntrySummary.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteBlogEntry : RemoteBlogEntrySummary
	{
		
		private string contentField;

		
		/// <remarks/>
		public string content
		{
			get
			{
				return this.contentField;
			}
			set
			{
				this.contentField = value;
			}
		}

		/// <remarks/>
		public int version
		{
			get
			{
				return this.versionField;
			}
			set
			{
				this.versionField = value;
			}
		}
		private int versionField;
	}
}

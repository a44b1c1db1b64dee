/*
 * Page summary data holder that adds a parent page id, a version number and a list of ancestor ids
 * to the fields of AbstractRemotePageSummary.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemotePageSummary : AbstractRemotePageSummary
	{
		/// <summary>
		/// A long, so a page with no parent set reads 0.
		/// </summary>
		private long parentIdField;
		private int versionField;

		/// <summary>
		/// Ancestor ids are kept as strings, unlike the long parentId; the array is null until
		/// assigned.
		/// </summary>
		private string[] AnsistorIdsField;
		public string[] ansistorIds
		{
			get
			{
				return this.AnsistorIdsField;
			}
			set
			{
				this.AnsistorIdsField = value;
			}
		}
		/// <remarks/>
		public long parentId
		{
			get
			{
				return this.parentIdField;
			}
			set
			{
				this.parentIdField = value;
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
	}
}

/*
 * Data holder for one label: a numeric id, a name, a namespace string and an owner.
 */
namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteLabel
	{
		/// <summary>
		/// A long, so an unset id reads as 0.
		/// </summary>
		private long idField;

		private string nameField;

		private string namespaceField;

		private string ownerField;

		/// <remarks/>
		public long id
		{
			get
			{
				return this.idField;
			}
			set
			{
				this.idField = value;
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
		public string @namespace
		{
			get
			{
				return this.namespaceField;
			}
			set
			{
				this.namespaceField = value;
			}
		}

		/// <remarks/>
		public string owner
		{
			get
			{
				return this.ownerField;
			}
			set
			{
				this.ownerField = value;
			}
		}
	}
}

/*
 * Data holder for one entry in a page's history: the page id, when and by whom it was changed, and
 * the version number.
 */
using System;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemotePageHistory
	{
		private long idField;
		/// <summary>
		/// Nullable, so an entry without a modification time holds null.
		/// </summary>
		private System.Nullable<System.DateTime> modifiedField;
		private string modifierField;
		/// <summary>
		/// An int that reads 0 when no version was supplied.
		/// </summary>
		private int versionField;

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
		public System.Nullable<System.DateTime> modified
		{
			get
			{
				return this.modifiedField;
			}
			set
			{
				this.modifiedField = value;
			}
		}

		/// <remarks/>
		public string modifier
		{
			get
			{
				return this.modifierField;
			}
			set
			{
				this.modifierField = value;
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

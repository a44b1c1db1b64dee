/*
 * Plain data holder for one comment: body text, creation and modification stamps, the users
 * involved, its own id, the page and parent it belongs to, a title and a URL. Each property only
 * reads or writes its backing field, with no checks or conversion. The numeric ids are value
 * types, so an object that was never filled in reports 0 for them rather than null. The
 * timestamps, however, stay null until set.
 */
using System;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteComment 
	{
		private string contentField;

		/// <summary>
		/// Nullable, so a comment with no known creation time holds null instead of a default
		/// DateTime.
		/// </summary>
		private System.Nullable<System.DateTime> createdField;

		private string creatorField;

		/// <summary>
		/// A long that is never set reads as 0, so 0 cannot be told apart from an unset id.
		/// </summary>
		private long idField;

		/// <summary>
		/// Like created, null when no modification time was supplied.
		/// </summary>
		private System.Nullable<System.DateTime> modifiedField;

		private string modifierField;

		/// <summary>
		/// Links the comment to its page; 0 when never set.
		/// </summary>
		private long pageIdField;

		/// <summary>
		/// Same default-to-0 rule as pageId when no parent id was given.
		/// </summary>
		private long parentIdField;

		private string titleField;

		private string urlField;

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
		public System.Nullable<System.DateTime> created
		{
			get
			{
				return this.createdField;
			}
			set
			{
				this.createdField = value;
			}
		}

		/// <remarks/>
		public string creator
		{
			get
			{
				return this.creatorField;
			}
			set
			{
				this.creatorField = value;
			}
		}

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
		public long pageId
		{
			get
			{
				return this.pageIdField;
			}
			set
			{
				this.pageIdField = value;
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
		public string title
		{
			get
			{
				return this.titleField;
			}
			set
			{
				this.titleField = value;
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

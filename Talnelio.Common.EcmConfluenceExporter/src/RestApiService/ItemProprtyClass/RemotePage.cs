/*
 * Full page data holder that extends RemotePageSummary, which supplies the parent id, version and
 * ancestor ids, with the page body, a content status, creation and modification stamps, creator
 * and modifier names, a web URL and two flags. Each property only reads or writes its backing
 * field. The two flags are plain bools, so an unset object reports false for both, and the
 * nullable dates report null.
 */
using System;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemotePage : RemotePageSummary
	{
		/// <summary>
		/// Backs weburl; stored as given, with no URL validation.
		/// </summary>
		private string weburlField;
		private string contentField;
		private string contentStatusField;

		/// <summary>
		/// Nullable, so a missing creation time stays null instead of becoming a default DateTime.
		/// </summary>
		private System.Nullable<System.DateTime> createdField;

		private string creatorField;

		/// <summary>
		/// A plain bool, so it reads false unless explicitly set.
		/// </summary>
		private bool currentField;

		/// <summary>
		/// Defaults to false like current; nothing here keeps it in step with RemoteSpace.homePage.
		/// </summary>
		private bool homePageField;

		/// <summary>
		/// Nullable for the same reason as createdField.
		/// </summary>
		private System.Nullable<System.DateTime> modifiedField;

		private string modifierField;
		public string weburl
		{
			get
			{
				return this.weburlField;
			}
			set
			{
				this.weburlField = value;
			}
		}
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
		public string contentStatus
		{
			get
			{
				return this.contentStatusField;
			}
			set
			{
				this.contentStatusField = value;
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
		public bool current
		{
			get
			{
				return this.currentField;
			}
			set
			{
				this.currentField = value;
			}
		}

		/// <remarks/>
		public bool homePage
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
	}
}

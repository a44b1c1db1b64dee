/*
 * Blog entry summary data holder that adds an author string and an optional publish date to the
 * fields inherited from AbstractRemotePageSummary.
 */
using System;

namespace Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2
{
	public class RemoteBlogEntrySummary : AbstractRemotePageSummary
	{
		private string authorField;

		/// <summary>
		/// Nullable, so an entry with no publish date holds null here rather than a default
		/// DateTime value.
		/// </summary>
		private System.Nullable<System.DateTime> publishDateField;

		/// <remarks/>
		public string author
		{
			get
			{
				return this.authorField;
			}
			set
			{
				this.authorField = value;
			}
		}

		/// <remarks/>
		public System.Nullable<System.DateTime> publishDate
		{
			get
			{
				return this.publishDateField;
			}
			set
			{
				this.publishDateField = value;
			}
		}
	}
}

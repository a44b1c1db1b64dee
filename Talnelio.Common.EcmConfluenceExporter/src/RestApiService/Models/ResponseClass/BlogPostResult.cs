/*
 * Response wrapper holding an array of blog entry summaries.
 */
namespace Talnelio.Common.EcmConfluenceExporter.RestApiService.Models.ResponseClass
{
	public class BlogPostResult 
	{
		public R_RemoteBlogEntrySummary[] results { get; set; }
	}
}

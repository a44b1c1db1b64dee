/*
 * Builds the item URL for a remote page or page summary from a base URL, the page's space and its
 * title.
 */
using System.Web;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;

namespace Talnelio.Common.EcmConfluenceExporter.Extensions
{
    public static class RemotePageExtensions
    {
        /// <summary>
        /// Only the title is URL-encoded, and the space is inserted as is; for example, base "B",
        /// space "DOC" and title "My Page" give "B/DOC/WikiPage/My+Page.aspx".
        /// </summary>
        public static string GetItemUrl(this RemotePageSummary page, string baseUrl)
        {
            return baseUrl + "/" + page.space + "/WikiPage/" + HttpUtility.UrlEncode(page.title) + ".aspx";
        }

        public static string GetItemUrl(this RemotePage page, string baseUrl)
        {
            return baseUrl + "/" + page.space + "/WikiPage/" + HttpUtility.UrlEncode(page.title) + ".aspx";
        }
    }
}

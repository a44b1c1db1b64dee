/*
 * Declares every IConfluenceSoapapiService member as abstract, plus GetGroups, so a concrete
 * subclass must supply each remote call. Credentials go straight to ConfluenceServiceBase, which
 * also leaves Login and Logout abstract. A usable service must therefore implement the query
 * methods as well as the session methods.
 */
using System.Collections.Generic;
using Talnelio.Common.EcmConfluenceExporter.Authentication;
using Talnelio.Common.EcmConfluenceExporter.ConfluenceAPIWebsServiceVersion2;


namespace Talnelio.Common.EcmConfluenceExporter.APIService
{
    public abstract class ConfluenceAPIService : ConfluenceServiceBase, IConfluenceSoapapiService
    {
        /// <summary>
        /// The base constructor reads BaseUrl, UserName and Password at once, so authentication and
        /// its BaseUrl must be non-null here. A null BaseUrl fails on TrimEnd.
        /// </summary>
        protected ConfluenceAPIService(IAuthentication authentication) : base(authentication)
        {
        }

        public abstract RemoteSpace GetSpace(string space);
        public abstract RemoteSpaceSummary[] GetSpaces();
        public abstract string[] GetActiveUsers(bool viewAll);
        /// <summary>
        /// GetGroups is not part of IConfluenceSoapapiService, so callers holding only the
        /// interface cannot reach it.
        /// </summary>
        public abstract string[] GetGroups();
        public abstract RemoteAttachment GetAttachment(long id, string fileName, int version);
        public abstract byte[] GetAttachmentData(long id, string attachmentName, int docVersion);
        public abstract RemoteAttachment[] GetAttachments(long id);
        public abstract RemoteBlogEntrySummary[] GetBlogEntries(string spaceKey);
        public abstract RemoteBlogEntry GetBlogEntry(long id);
        public abstract RemoteBlogEntry GetBlogEntryByDateAndTitle(string spaceKey, int year, int month, int day,
            string blogTitle);
        public abstract RemotePageSummary[] GetChildren(long id);
        public abstract RemoteComment[] GetComments(long id);
        public abstract RemoteContentPermissionSet[] GetContentPermissionSets(long id);
        public abstract RemoteLabel[] GetLabelsById(long id);
        public abstract RemotePage GetPage(long id);
        /// <summary>
        /// Shares its signature shape with GetPageBySpacekeyAndPageTitle below, but each is a
        /// separate abstract member that subclasses implement on their own.
        /// </summary>
        public abstract RemotePage GetPage(string spaceKey, string pageName);
        public abstract RemotePage GetPageBySpacekeyAndPageTitle(string spaceKey, string title);
        public abstract RemotePageHistory[] GetPageHistory(long id);
        public abstract RemotePageSummary[] GetPages(string spaceKey);
        public abstract IEnumerable<string> GetPermissionsForUser(string spaceKey, string userName);
        public abstract RemoteUser GetUser(string id);
        public abstract RemoteConfluenceUser GetUserByKey(string userkey);
        public abstract bool HasGroup(string id);
        public abstract bool HasUser(string id);
        public abstract string RenderContent(string spaceKey, long id);
        public abstract string RenderContent(string spaceKey, long id, string content);
    }
}
